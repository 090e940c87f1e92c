Placeholder: the template selection control only reads this file's name.
